/*
 * Drives the sync server over loopback. Each test gets its own MIROLIX_SocketServer with a
 * MIROLIX_SyncServer attached, on a port from FreePort, and talks to it through
 * MIROLIX_LiveDataSet clients. The constructor starts the server and blocks in WaitForListener
 * until a TCP connect succeeds, and Dispose stops it. Ask, Wire and CreateMessage build outgoing
 * messages, and Destination and the server's Devices list read back what the server recorded. Test
 * parallelization is switched off for the assembly, so only one test's server runs at a time.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MIROLIX;
using MIROLIX.Data;
using MIROLIX.Helpers;
using MIROLIX.IO;
using MIROLIX.Net;
using MIROLIX.TracerPlus.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MIROLIX.Tests
{
    /// <summary>
    /// The sync server as the program joins it, on a free loopback port, with
    /// MIROLIX_LiveDataSet as the client.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class once per test, so every test starts with a fresh server and
        /// ends with Dispose stopping it.
        /// </summary>
        private MIROLIX_SocketServer m_pServer;

        public ServerTests()
        {
            m_pServer = new MIROLIX_SocketServer(false);
            m_pServer.ListenIPAddress = IPAddress.Loopback;
            m_pServer.ListenPort = FreePort();
            // The MIROLIX_SyncServer instance is not stored; the tests read its results back
            // through m_pServer.
            new MIROLIX_SyncServer(m_pServer);
            m_pServer.startServer();
            // The connect probe in WaitForListener may itself count as a client, so the loop below
            // waits up to 100 × 20 ms = 2 s for ClientCount to drop back to zero before a test
            // begins counting its own clients.
            WaitForListener(m_pServer.ListenPort);
            for (int i = 0; (i < 100) && (m_pServer.ServerStatus.ClientCount > 0); i++)
            {
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            m_pServer.stopServer();
        }

        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port; its number is read, and the listener
        /// is released so the server can bind it.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener pProbe = new TcpListener(IPAddress.Loopback, 0);
            pProbe.Start();
            int nPort = ((IPEndPoint)pProbe.LocalEndpoint).Port;
            pProbe.Stop();
            return nPort;
        }

        /// <summary>
        /// Up to 100 connect attempts, 100 ms apart (about 10 s); it returns on the first success
        /// and returns quietly after the last failure, leaving the caller's next step to fail.
        /// </summary>
        internal static void WaitForListener(int nPort)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient pProbe = new TcpClient())
                    {
                        pProbe.Connect(IPAddress.Loopback, nPort);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// ProcessID 7 here is the key that Destination(7) and the program test's "process 7"
        /// output depend on.
        /// </summary>
        private MIROLIX_LiveDataSet NewClient(string sDeviceId)
        {
            MIROLIX_LiveDataSet pClient = new MIROLIX_LiveDataSet();
            pClient.EventLogger = new MIROLIX_EventLogger();
            pClient.Port = m_pServer.ListenPort;
            pClient.DeviceID = sDeviceId;
            pClient.DeviceModel = "MC3000";
            pClient.ProcessID = 7;
            return pClient;
        }

        /// <summary>
        /// Arguments are item/qty pairs, so Table("apple", "3", "pear", "") yields two rows; an odd
        /// count throws at aRow[i + 1].
        /// </summary>
        private static DataTable Table(params string[] aRow)
        {
            DataTable pTable = new DataTable();
            pTable.Columns.Add("Item");
            pTable.Columns.Add("Qty");
            for (int i = 0; i < aRow.Length; i += 2)
            {
                pTable.Rows.Add(aRow[i], aRow[i + 1]);
            }
            return pTable;
        }

        /// <summary>
        /// createMessage has to run before sendData so the request is built; Assert.IsType then
        /// demands the reply be exactly T, not a subtype, and returns it already cast.
        /// </summary>
        private static T Ask<T>(MIROLIX_LiveDataSet pClient, TPC_Msg_Base pRequest) where T : TPC_Msg_Base
        {
            pRequest.createMessage();
            Assert.True(pClient.sendData(pRequest));
            return Assert.IsType<T>(pClient.getNextMessageFromStream());
        }

        /// <summary>
        /// Find returns null when no process has that ID, and the property access then throws.
        /// </summary>
        private MIROLIX_DataSet Destination(int nProcessID)
        {
            return m_pServer.SyncProcesses.Find(p => p.ProcessID == nProcessID).DataSet_Dest;
        }

        [Fact]
        public void LivePushIsMergedIntoTheProcessDestinationAndASecondPushAppends()
        {
            MIROLIX_LiveDataSet pClient = NewClient("dev-1");
            // The rows cover a plain value, an empty quantity and markup characters, to check that
            // each survives transport.
            Assert.True(pClient.sendDataTable(Table("apple", "3", "pear", "", "<plum> & 'fig'", "7"), true));
            // A live push does not leave the client logged in afterwards.
            Assert.False(pClient.LoggedIn);
            // A second client with the same device ID pushes to the same process.
            Assert.True(NewClient("dev-1").sendDataTable(Table("kiwi", "1"), true));

            MIROLIX_DataSet pDest = Destination(7);
            // 3 rows from the first push plus 1 from the second gives 4, appended in push order.
            Assert.Equal(4, pDest.Rows.Count);
            Assert.Equal(new object[] { "apple", "3" }, pDest.Rows[0].ItemArray);
            // The empty quantity comes back as DBNull rather than an empty string.
            Assert.Equal(new object[] { "pear", DBNull.Value }, pDest.Rows[1].ItemArray);
            Assert.Equal(new object[] { "<plum> & 'fig'", "7" }, pDest.Rows[2].ItemArray);
            Assert.Equal(new object[] { "kiwi", "1" }, pDest.Rows[3].ItemArray);
        }

        [Fact]
        public void LivePushFailsWhenTheDataResponseCannotBeSent()
        {
            // The server closes each connection as soon as it has asked for the data.
            m_pServer.ClientDataSent += delegate (object sender, TcpClient pConnection, byte[] pData, int nDataLen)
            {
                // The outgoing bytes are decoded as ASCII, and only a message carrying id="020"
                // triggers the close.
                string sSent = System.Text.Encoding.ASCII.GetString(pData, 0, nDataLen);
                if (sSent.StartsWith("<msg ") && sSent.Contains("id=\"020\""))
                {
                    pConnection.Close();
                }
            };
            MIROLIX_LiveDataSet pClient = NewClient("dev-10");
            // Both overloads are tried: the table argument here, and DataStore with the
            // parameterless call below.
            Assert.False(pClient.sendDataTable(Table("apple", "3"), true));
            pClient.DataStore = Table("pear", "2");
            Assert.False(pClient.sendDataTable());
            Assert.False(pClient.LoggedIn);
        }

        [Fact]
        public void LoginKeepsTheDeviceAndLogoutStopsItAndClosesTheConnection()
        {
            MIROLIX_LiveDataSet pClient = NewClient("dev-2");
            Assert.True(pClient.loginToTPCServer());
            MIROLIX_Device_IP pDevice = m_pServer.Devices.Find(d => d.Name == "dev-2");
            Assert.True(pDevice.Started);
            Assert.Equal("MC3000", pDevice.DeviceType);
            // The device's host and port come from the client's side of the connection, so the
            // expected port is the client's local endpoint.
            Assert.Equal("127.0.0.1", pDevice.HostName);
            Assert.Equal((uint)((IPEndPoint)pClient.TCPClient.Client.LocalEndPoint).Port, pDevice.Port);

            TcpClient pConnection = pClient.TCPClient;
            // The connection is captured first so it can be read after logout.
            pClient.sendData(CreateMessage(new TPC_Msg_Logout(pClient)));
            // A Read returning 0 bytes means the server has closed the connection.
            Assert.Equal(0, pConnection.GetStream().Read(new byte[16], 0, 16));
            Assert.False(pDevice.Started);
        }

        [Fact]
        public void StatusReplyReportsTheLiveCounters()
        {
            MIROLIX_LiveDataSet pClient = NewClient("dev-3");
            Assert.True(pClient.loginToTPCServer());
            TPC_Msg_StatusResponse pStatus = Ask<TPC_Msg_StatusResponse>(pClient, new TPC_Msg_StatusRequest(pClient));

            Assert.Equal(eMIROLIX_ServerState.Running, m_pServer.ServerStatus.ServerState);
            // Only the test client is counted, because the constructor waited for the probe
            // connection to go away.
            Assert.Equal(1, pStatus.ServerStatus.ClientCount);
            // Nothing reaches the server after the status request is counted, so the BytesIn in
            // the reply matches the live counter.
            Assert.Equal(m_pServer.ServerStatus.BytesIn, pStatus.ServerStatus.BytesIn);
            Assert.True(pStatus.ServerStatus.BytesOut > 0);
            // Two processed messages: the login and the status request of this one session.
            Assert.Equal(2, m_pServer.ServerStatus.MessagesProcessed);
        }

        [Fact]
        public void UnknownHeaderGetsTheErrorReplyAndTheStreamStaysInStep()
        {
            MIROLIX_LiveDataSet pClient = NewClient("dev-4");
            Assert.True(pClient.loginToTPCServer());
            // The header announces a PostData message of 5 bytes, and 5 raw bytes follow it.
            TPC_Msg_Header pHeader = new TPC_Msg_Header(pClient);
            pHeader.PendingMsgType = eTPC_MsgType.Data;
            pHeader.PendingMsgID = eTPC_MsgID.PostData;
            pHeader.PendingMsgLength = 5;
            pHeader.createMessage();
            pClient.sendData(pHeader);
            // The server has to consume exactly these 5 bytes after rejecting the header, or the
            // next request would be parsed from the wrong offset.
            pClient.TCPClient.GetStream().Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);

            TPC_Msg_Error pError = Assert.IsType<TPC_Msg_Error>(pClient.getNextMessageFromStream());
            Assert.StartsWith("Invalid or unknown Message Header: PostData", pError.ErrorMessage);
            // A well-formed status reply here shows the stream is still in step after the error.
            Ask<TPC_Msg_StatusResponse>(pClient, new TPC_Msg_StatusRequest(pClient));
        }

        [Fact]
        public void CommandsAnswerAboutTheServerDevices()
        {
            MIROLIX_LiveDataSet pClient = NewClient("dev-5");
            Assert.True(pClient.loginToTPCServer());

            TPC_Msg_CommandRequest pRequest = new TPC_Msg_CommandRequest(pClient);
            // A request with no CommandType set gets the device list; dev-5 is the only device, so
            // it sits at index 0.
            TPC_Msg_CommandResponse_DeviceList pList = Ask<TPC_Msg_CommandResponse_DeviceList>(pClient, pRequest);
            Assert.Equal("dev-5", pList.DeviceList[0].Name);
            Assert.True(pList.DeviceList[0].Started);

            pRequest = new TPC_Msg_CommandRequest(pClient);
            pRequest.CommandType = eTPC_CommandRequestType.GetVersion;
            Assert.Equal(m_pServer.ServerVersion, Ask<TPC_Msg_CommandResponse_Version>(pClient, pRequest).Version);

            pRequest = new TPC_Msg_CommandRequest(pClient);
            pRequest.CommandType = eTPC_CommandRequestType.StartStopDevice;
            pRequest.ReaderId = pList.DeviceList[0].DeviceId;
            // Each StartStopDevice request toggles the device: the first stops it, the second
            // starts it, and the third stops it again.
            Assert.True(Ask<TPC_Msg_CommandResponse_StartStopDevice>(pClient, pRequest).Success);
            Assert.False(m_pServer.Devices[0].Started);
            pRequest.RawStreamData = null;
            Assert.True(Ask<TPC_Msg_CommandResponse_StartStopDevice>(pClient, pRequest).Success);
            Assert.True(m_pServer.Devices[0].Started);
            pRequest.RawStreamData = null;
            Assert.True(Ask<TPC_Msg_CommandResponse_StartStopDevice>(pClient, pRequest).Success);

            pRequest = new TPC_Msg_CommandRequest(pClient);
            pRequest.CommandType = eTPC_CommandRequestType.GetDeviceStatus;
            pRequest.ReaderId = 0;
            // After the three toggles the device is stopped, so Running is false.
            Assert.False(Ask<TPC_Msg_CommandResponse_DeviceStatus>(pClient, pRequest).Running);

            pRequest = new TPC_Msg_CommandRequest(pClient);
            pRequest.CommandType = eTPC_CommandRequestType.GetDeviceLastLoginMsg;
            pRequest.ReaderId = 0;
            // The device keeps the text of its last login reply.
            Assert.Equal("Login approved.", Ask<TPC_Msg_CommandResponse_DeviceLastLoginMsg>(pClient, pRequest).Message);
        }

        [Fact]
        public void RestartRequestRestartsTheListener()
        {
            MIROLIX_LiveDataSet pClient = NewClient("dev-6");
            Assert.True(pClient.loginToTPCServer());
            TcpListener pOldListener = m_pServer.TCPListener;
            pClient.sendData(CreateMessage(new TPC_Msg_RestartServerRequest(pClient)));
            // The restart is asynchronous, so the test polls up to 100 × 50 ms = 5 s for
            // TCPListener to be replaced.
            for (int i = 0; (i < 100) && (m_pServer.TCPListener == pOldListener); i++)
            {
                Thread.Sleep(50);
            }
            Assert.NotSame(pOldListener, m_pServer.TCPListener);
            WaitForListener(m_pServer.ListenPort);
            Assert.True(NewClient("dev-7").loginToTPCServer());

            // A second server on the same port fails to start, which shows the restarted listener
            // holds the port.
            MIROLIX_SocketServer pSecond = new MIROLIX_SocketServer(false);
            pSecond.ListenIPAddress = IPAddress.Loopback;
            pSecond.ListenPort = m_pServer.ListenPort;
            Assert.False(pSecond.startServer());
        }

        [Fact]
        public void HandlerReadsMessagesSplitAcrossReadsAndSharingOne()
        {
            // A private listener provides a real server-side socket, so the handler is fed through
            // FireClientDataReceived instead of the server's accept loop, and its replies reach
            // the client's stream.
            TcpListener pListener = new TcpListener(IPAddress.Loopback, 0);
            pListener.Start();
            MIROLIX_LiveDataSet pClient = NewClient("dev-8");
            pClient.TCPClient = new TcpClient();
            pClient.TCPClient.Connect(IPAddress.Loopback, ((IPEndPoint)pListener.LocalEndpoint).Port);
            TcpClient pServerSide = pListener.AcceptTcpClient();
            pListener.Stop();
            // The handler is constructed for the server-side connection; its reference is not
            // kept.
            new TPC_MsgHandler(m_pServer, pServerSide);

            byte[] aLogin = Wire(new TPC_Msg_LoginRequest(pClient));
            // Only the first 20 bytes are delivered, so the handler has to buffer the partial
            // login until the rest arrives.
            m_pServer.FireClientDataReceived(pServerSide, aLogin, 20);
            byte[] aRest = new byte[aLogin.Length - 20];
            Array.Copy(aLogin, 20, aRest, 0, aRest.Length);
            m_pServer.FireClientDataReceived(pServerSide, aRest, aRest.Length);
            Assert.IsType<TPC_Msg_LoginResponse>(pClient.getNextMessageFromStream());

            byte[] aStatus = Wire(new TPC_Msg_StatusRequest(pClient));
            byte[] aTwo = new byte[aStatus.Length * 2];
            aStatus.CopyTo(aTwo, 0);
            aStatus.CopyTo(aTwo, aStatus.Length);
            // Two status requests in one buffer have to produce two separate replies.
            m_pServer.FireClientDataReceived(pServerSide, aTwo, aTwo.Length);
            Assert.IsType<TPC_Msg_StatusResponse>(pClient.getNextMessageFromStream());
            Assert.IsType<TPC_Msg_StatusResponse>(pClient.getNextMessageFromStream());
        }

        [Fact]
        public void ProgramServesAPushOnThePortItIsGiven()
        {
            int nPort = FreePort();
            // Runs the program's own assembly under mono with the port as its argument, so mono
            // has to be on the path.
            ProcessStartInfo pStart = new ProcessStartInfo("mono", "\"" + typeof(MIROLIX_SyncServer).Assembly.Location + "\" " + nPort);
            pStart.UseShellExecute = false;
            pStart.RedirectStandardOutput = true;
            Process pProgram = Process.Start(pStart);
            try
            {
                WaitForListener(nPort);
                MIROLIX_LiveDataSet pClient = NewClient("dev-9");
                pClient.Port = nPort;
                Assert.True(pClient.sendDataTable(Table("apple", "3"), true));
                string sLine;
                // Reads standard output until a line contains "Merged"; if the program exits
                // first, ReadLine returns null and Contains throws.
                while (!(sLine = pProgram.StandardOutput.ReadLine()).Contains("Merged"))
                {
                }
                Assert.Contains("Merged 1 row(s) into process 7", sLine);
            }
            finally
            {
                // The child process is killed even when an assertion fails, so it does not keep
                // the port.
                pProgram.Kill();
            }
        }

        /// <summary>
        /// Returns the same message after building it, so it can be passed inline to sendData.
        /// </summary>
        private static TPC_Msg_Base CreateMessage(TPC_Msg_Base pMsg)
        {
            pMsg.createMessage();
            return pMsg;
        }

        /// <summary>
        /// Produces the bytes a client would write, the header from createHeaderMessage followed by
        /// the body, so tests can split or repeat them.
        /// </summary>
        private static byte[] Wire(TPC_Msg_Base pMsg)
        {
            pMsg.createMessage();
            byte[] aHeader = pMsg.createHeaderMessage().RawStreamData.ToArray();
            byte[] aBody = pMsg.RawStreamData.ToArray();
            byte[] aAll = new byte[aHeader.Length + aBody.Length];
            aHeader.CopyTo(aAll, 0);
            aBody.CopyTo(aAll, aHeader.Length);
            return aAll;
        }
    }
}
