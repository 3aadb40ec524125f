/*
 * Checks that each wire message reads back what it writes. Every case goes through RoundTrip,
 * which builds the message and writes the header that the message itself produces. It loads that
 * header into a fresh header message on the shared handler and processes it, so the handler's
 * NextExpectedMessage becomes an instance of the announced type. That instance then loads and
 * processes the original body and is returned for field-by-field comparison. The header must be
 * processed before the body, because the reading instance comes only from the handler. A last case
 * feeds the header content it cannot use and checks that an error reply is left.
 */
using System.Data;
using MIROLIX.Data;
using MIROLIX.IO;
using MIROLIX.Net;
using MIROLIX.TracerPlus.IO;
using Xunit;

namespace MIROLIX.Tests
{
    /// <summary>
    /// Every wire message read back from its own output, behind its own header.
    /// </summary>
    public class MessageTests
    {
        /// <summary>
        /// Shared owner of every message in a test. Processing a header stores the next expected
        /// message on it, and the status case reads its socket server's status. xUnit builds a new
        /// instance of this class for each test, so nothing set here carries over between tests.
        /// </summary>
        private TPC_MsgHandler m_pOwner = new TPC_MsgHandler(new MIROLIX_SocketServer(false), null);

        /// <summary>
        /// Returns the instance the header chose, never the one passed in, so every later assert
        /// checks values that went through the wire form. Fails the test if any write, load or
        /// process step returns false.
        /// </summary>
        private T RoundTrip<T>(TPC_Msg_Base pMsg) where T : TPC_Msg_Base
        {
            Assert.True(pMsg.createMessage());
            TPC_Msg_Header pHeader = new TPC_Msg_Header(m_pOwner);
            byte[] aHeader = pMsg.createHeaderMessage().RawStreamData.ToArray();
            // A fresh header knows its Length before any bytes are loaded, and that Length must
            // equal the size of the header the message wrote.
            Assert.Equal(pHeader.Length, aHeader.Length);
            Assert.True(pHeader.load(aHeader, -1));
            // Processing the header is what puts the body reader on the handler; without this step
            // NextExpectedMessage would not be an instance of T.
            Assert.True(pHeader.processMessage());

            // Assert.IsType fails if the header maps to a different message class, and hands back
            // the typed instance.
            T pRead = Assert.IsType<T>(m_pOwner.NextExpectedMessage);
            // The body length the header announced must equal the number of body bytes actually
            // written.
            Assert.Equal(pMsg.RawStreamData.Length, pRead.Length);
            Assert.True(pRead.load(pMsg.RawStreamData.ToArray(), -1));
            Assert.True(pRead.processMessage());
            return pRead;
        }

        [Fact]
        public void SystemMessagesReadBackTheirOwnOutput()
        {
            TPC_Msg_LoginRequest pLogin = new TPC_Msg_LoginRequest(m_pOwner);
            pLogin.DeviceID = "D1";
            pLogin.DeviceModel = "MC3000";
            pLogin.DeviceScreenWidth = 240;
            pLogin.LiveMode = true;
            pLogin.EncryptionSupported = false;
            TPC_Msg_LoginRequest pLoginRead = RoundTrip<TPC_Msg_LoginRequest>(pLogin);
            Assert.Equal("D1", pLoginRead.DeviceID);
            Assert.Equal("MC3000", pLoginRead.DeviceModel);
            Assert.Equal(240, pLoginRead.DeviceScreenWidth);
            Assert.True(pLoginRead.LiveMode);
            Assert.False(pLoginRead.EncryptionSupported);

            TPC_Msg_LoginResponse pResponse = new TPC_Msg_LoginResponse(m_pOwner);
            pResponse.Approved = true;
            pResponse.ServerVersion = "1.2.3.4";
            TPC_Msg_LoginResponse pResponseRead = RoundTrip<TPC_Msg_LoginResponse>(pResponse);
            Assert.True(pResponseRead.Approved);
            Assert.Equal("1.2.3.4", pResponseRead.ServerVersion);

            // The status response carries the handler's socket server status, so the values to
            // expect are placed there before the request is round-tripped.
            m_pOwner.SocketServer.ServerStatus.BytesIn = 1234;
            m_pOwner.SocketServer.ServerStatus.ClientCount = 3;
            TPC_Msg_StatusRequest pStatusRequest = RoundTrip<TPC_Msg_StatusRequest>(new TPC_Msg_StatusRequest(m_pOwner));
            // The request's ResponseMessage is itself sent through RoundTrip, so the reply is also
            // checked in its wire form.
            TPC_Msg_StatusResponse pStatus = RoundTrip<TPC_Msg_StatusResponse>(pStatusRequest.ResponseMessage);
            // NotSame shows the read status is a separate object rebuilt from the body, not the
            // live server status.
            Assert.NotSame(m_pOwner.SocketServer.ServerStatus, pStatus.ServerStatus);
            Assert.Equal(1234, pStatus.ServerStatus.BytesIn);
            Assert.Equal(3, pStatus.ServerStatus.ClientCount);

            TPC_Msg_Error pError = new TPC_Msg_Error(m_pOwner);
            // Angle brackets and a CR LF pair in the text must survive the encoding unchanged.
            pError.ErrorMessage = "bad <thing>\r\non two lines";
            Assert.Equal("bad <thing>\r\non two lines", RoundTrip<TPC_Msg_Error>(pError).ErrorMessage);

            TPC_Msg_BeginSyncResponse pBegin = new TPC_Msg_BeginSyncResponse(m_pOwner);
            pBegin.ProcessCount = 4;
            Assert.Equal(4, RoundTrip<TPC_Msg_BeginSyncResponse>(pBegin).ProcessCount);

            // Nothing is set on these messages, so each round trip checks only that the header
            // maps to the right type and that the body loads and processes.
            RoundTrip<TPC_Msg_OK>(new TPC_Msg_OK(m_pOwner));
            RoundTrip<TPC_Msg_HeartBeat>(new TPC_Msg_HeartBeat(m_pOwner));
            RoundTrip<TPC_Msg_Logout>(new TPC_Msg_Logout(m_pOwner));
            RoundTrip<TPC_Msg_RestartServerRequest>(new TPC_Msg_RestartServerRequest(m_pOwner));
            RoundTrip<TPC_Msg_SyncComplete>(new TPC_Msg_SyncComplete(m_pOwner));
        }

        [Fact]
        public void SyncRequestReadsBackItsFiltersLimitsSortOrdersAndFieldOverrides()
        {
            TPC_Msg_SyncRequest pRequest = new TPC_Msg_SyncRequest(m_pOwner);
            pRequest.IsCradled = true;
            pRequest.ProfileID = 2;
            pRequest.ProcessID = 9;
            MIROLIX_SyncProcessFilter pFilter = new MIROLIX_SyncProcessFilter();
            pFilter.ProcessId = 9;
            pFilter.FilterId = 1;
            pFilter.FieldIndex = 3;
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.Greater_Than;
            pFilter.FilterValue = "10";
            pRequest.SyncFilters.Add(pFilter);
            MIROLIX_SyncProcessLimit pLimit = new MIROLIX_SyncProcessLimit();
            pLimit.StartRow = 5;
            pLimit.Limit = 20;
            pRequest.SyncLimits.Add(pLimit);
            MIROLIX_SyncOverrideField pOverride = new MIROLIX_SyncOverrideField();
            pOverride.SyncProcessId = 9;
            pOverride.SyncField.FieldIndex = 4;
            pOverride.SyncField.Name = "Price";
            pRequest.SyncFieldOverrides.Add(pOverride);
            MIROLIX_SyncProcessSortBy pSortBy = new MIROLIX_SyncProcessSortBy();
            pSortBy.FieldIndex = 1;
            pSortBy.SortType = eMIROLIX_SortBy.sbSortDescending;
            pRequest.SyncSortBys.Add(pSortBy);

            TPC_Msg_SyncRequest pRead = RoundTrip<TPC_Msg_SyncRequest>(pRequest);
            Assert.True(pRead.IsCradled);
            Assert.Equal(2, pRead.ProfileID);
            Assert.Equal(9, pRead.ProcessID);
            // FilterType is never set on the request, yet it reads back as AND.
            Assert.Equal(eMIROLIX_DataSetFilterType.AND, pRead.FilterType);
            MIROLIX_SyncProcessFilter pFilterRead = Assert.Single(pRead.SyncFilters);
            Assert.Equal(new object[] { 9, 1, 3, eMIROLIX_ComparisonOperator.Greater_Than, "10" },
                new object[] { pFilterRead.ProcessId, pFilterRead.FilterId, pFilterRead.FieldIndex, pFilterRead.ComparisonOperator, pFilterRead.FilterValue });
            MIROLIX_SyncProcessLimit pLimitRead = Assert.Single(pRead.SyncLimits);
            Assert.Equal(5, pLimitRead.StartRow);
            Assert.Equal(20, pLimitRead.Limit);
            MIROLIX_SyncOverrideField pOverrideRead = Assert.Single(pRead.SyncFieldOverrides);
            Assert.Equal(9, pOverrideRead.SyncProcessId);
            Assert.Equal(4, pOverrideRead.SyncField.FieldIndex);
            Assert.Equal("Price", pOverrideRead.SyncField.Name);
            MIROLIX_SyncProcessSortBy pSortByRead = Assert.Single(pRead.SyncSortBys);
            Assert.Equal(1, pSortByRead.FieldIndex);
            Assert.Equal(eMIROLIX_SortBy.sbSortDescending, pSortByRead.SortType);

            // A hand-written body checks partial content: a filters element with OR but no filter
            // entries, an empty limits element, an override with only a process id, and a sort-by
            // with only a field index.
            pRead = new TPC_Msg_SyncRequest(m_pOwner);
            pRead.load(System.Text.Encoding.ASCII.GetBytes("<msg type=\"001\" id=\"001\"><md><filters flt_type=\"OR\" /><lms></lms>" +
                "<fld_ovrds><fld_ovrd proc_id=\"9\" /></fld_ovrds><sbys><sb f_idx=\"2\" /></sbys><proc_id>9</proc_id></md></msg>"), -1);
            Assert.True(pRead.processMessage());
            // Of the partial entries only the sort-by is kept, with field index 2. No filters,
            // limits or overrides are read, and the process id 9 after them is still read.
            Assert.Empty(pRead.SyncFilters);
            Assert.Empty(pRead.SyncLimits);
            Assert.Empty(pRead.SyncFieldOverrides);
            Assert.Equal(2, Assert.Single(pRead.SyncSortBys).FieldIndex);
            Assert.Equal(9, pRead.ProcessID);
        }

        [Fact]
        public void CommandMessagesReadBackTheirOwnOutput()
        {
            TPC_Msg_CommandRequest pRequest = new TPC_Msg_CommandRequest(m_pOwner);
            pRequest.CommandType = eTPC_CommandRequestType.GetDeviceStatus;
            pRequest.ReaderId = 2;
            pRequest.DeviceName = "Dock door";
            TPC_Msg_CommandRequest pRequestRead = RoundTrip<TPC_Msg_CommandRequest>(pRequest);
            Assert.Equal(eTPC_CommandRequestType.GetDeviceStatus, pRequestRead.CommandType);
            Assert.Equal(2, pRequestRead.ReaderId);
            Assert.Equal("Dock door", pRequestRead.DeviceName);

            TPC_Msg_CommandResponse_DeviceList pList = new TPC_Msg_CommandResponse_DeviceList(m_pOwner);
            MIROLIX_Device_IP pDevice = new MIROLIX_Device_IP();
            pDevice.Name = "D1";
            pDevice.HostName = "10.0.0.5";
            pDevice.Port = 1234;
            pDevice.Started = true;
            // A blank device goes first so that pDevice sits at position 1 of the list.
            pList.DeviceList.Add(new MIROLIX_Device_IP());
            pList.DeviceList.Add(pDevice);
            MIROLIX_Device_IP pDeviceRead = RoundTrip<TPC_Msg_CommandResponse_DeviceList>(pList).DeviceList[1];
            // DeviceId is never set on pDevice, yet it reads back as 1, its position in the list.
            // Port is compared as uint because object elements compare by type as well as value,
            // so a boxed int 1234 would not equal it.
            Assert.Equal(new object[] { 1, "D1", "10.0.0.5", (uint)1234, true },
                new object[] { pDeviceRead.DeviceId, pDeviceRead.Name, pDeviceRead.HostName, pDeviceRead.Port, pDeviceRead.Started });

            TPC_Msg_CommandResponse_Version pVersion = new TPC_Msg_CommandResponse_Version(m_pOwner);
            pVersion.Version = "2.0";
            Assert.Equal("2.0", RoundTrip<TPC_Msg_CommandResponse_Version>(pVersion).Version);

            TPC_Msg_CommandResponse_StartStopDevice pStartStop = new TPC_Msg_CommandResponse_StartStopDevice(m_pOwner);
            pStartStop.Success = true;
            Assert.True(RoundTrip<TPC_Msg_CommandResponse_StartStopDevice>(pStartStop).Success);

            TPC_Msg_CommandResponse_DeviceStatus pStatus = new TPC_Msg_CommandResponse_DeviceStatus(m_pOwner);
            pStatus.Running = true;
            Assert.True(RoundTrip<TPC_Msg_CommandResponse_DeviceStatus>(pStatus).Running);

            TPC_Msg_CommandResponse_DeviceLastLoginMsg pLastLogin = new TPC_Msg_CommandResponse_DeviceLastLoginMsg(m_pOwner);
            pLastLogin.Message = "Login approved.";
            Assert.Equal("Login approved.", RoundTrip<TPC_Msg_CommandResponse_DeviceLastLoginMsg>(pLastLogin).Message);
        }

        [Fact]
        public void DataMessagesReadBackTheirOwnOutput()
        {
            TPC_Msg_DataRequest pRequest = new TPC_Msg_DataRequest(m_pOwner);
            pRequest.SessionIndex = 2;
            pRequest.RecordsPerMsg = 25;
            pRequest.addSyncField(new DataColumn("Item"));
            TPC_Msg_DataRequest pRequestRead = RoundTrip<TPC_Msg_DataRequest>(pRequest);
            Assert.Equal(2, pRequestRead.SessionIndex);
            Assert.Equal(25, pRequestRead.RecordsPerMsg);
            Assert.Equal("Item", Assert.Single(pRequestRead.SyncFields).ColumnName);
            // A second request sets the update type and an update field instead; that update field
            // does not appear among SyncFields when read back.
            pRequest = new TPC_Msg_DataRequest(m_pOwner);
            pRequest.SyncUpdateType = eMIROLIX_SyncUpdateType.DeleteExisting;
            pRequest.addUpdateField("Key");
            pRequestRead = RoundTrip<TPC_Msg_DataRequest>(pRequest);
            Assert.Equal(eMIROLIX_SyncUpdateType.DeleteExisting, pRequestRead.SyncUpdateType);
            Assert.Empty(pRequestRead.SyncFields);

            TPC_Msg_DataResponse pResponse = new TPC_Msg_DataResponse(m_pOwner);
            // addSyncField takes a name, a field index and a data type. The read table keeps the
            // index and type as column extended properties, which are checked here on the second
            // column.
            pResponse.addSyncField("Field1", 1, eMIROLIX_ColExtendedProps_TPDataTypes.Text);
            pResponse.addSyncField("Field2", 2, eMIROLIX_ColExtendedProps_TPDataTypes.Image);
            pResponse.TotalRecords = 8;
            TPC_Msg_DataResponse pResponseRead = RoundTrip<TPC_Msg_DataResponse>(pResponse);
            Assert.Equal(8, pResponseRead.TotalRecords);
            Assert.Equal("Field2", pResponseRead.SyncTable.Columns[1].ColumnName);
            Assert.Equal(2, pResponseRead.SyncTable.Columns[1].ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_FIELDINDEX]);
            Assert.Equal(eMIROLIX_ColExtendedProps_TPDataTypes.Image, pResponseRead.SyncTable.Columns[1].ExtendedProperties[MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE]);

            TPC_Msg_DataRecords pRecords = new TPC_Msg_DataRecords(m_pOwner);
            pRecords.DataRows.Columns.Add("Item");
            // Photo is marked with the image and binary data types, and its values are given as
            // text that must come back unchanged.
            pRecords.DataRows.Columns.Add("Photo").ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_DATATYPE, eMIROLIX_ColExtendedProps_TPDataTypes.Image);
            pRecords.DataRows.Columns[1].ExtendedProperties.Add(MIROLIX_DataSet.COL_EXTENDEDPROP_ODBCDATATYPE, eMIROLIX_ColExtendedProps_ODBCDataTypes.Binary);
            pRecords.DataRows.Columns.Add("Qty", typeof(int));
            // Every column is also added as a sync field, so all three read back for each row.
            foreach (DataColumn pColumn in pRecords.DataRows.Columns)
            {
                pRecords.SyncFields.Add(pColumn);
            }
            // The ampersand checks escaping; Qty is an int column holding 7 in the first row and
            // null in the second.
            pRecords.DataRows.Rows.Add("a & b", "AQID", 7);
            pRecords.DataRows.Rows.Add("c", "CQ==", null);
            pRecords.RecordsInMessage = 2;
            TPC_Msg_DataRecords pRecordsRead = RoundTrip<TPC_Msg_DataRecords>(pRecords);
            Assert.Equal(2, pRecordsRead.RecordsInMessage);
            // Values read back as strings: the int 7 becomes "7" and the null becomes an empty
            // string.
            Assert.Equal(new object[] { "a & b", "AQID", "7" }, pRecordsRead.DataRows.Rows[0].ItemArray);
            Assert.Equal(new object[] { "c", "CQ==", "" }, pRecordsRead.DataRows.Rows[1].ItemArray);
            pRecords.UpdateFields.Add("Qty");
            // After Qty is named as an update field, the message is written again from a null raw
            // stream. The output then carries an updatefields element with Qty's column index 2
            // and the value 7 from the first row.
            pRecords.RawStreamData = null;
            pRecords.createMessage();
            Assert.Contains("<updatefields><fld f_idx=\"2\">7</fld></updatefields>", pRecords.getRawMessageAsString());

            TPC_Msg_DeleteData pDelete = new TPC_Msg_DeleteData(m_pOwner);
            pDelete.SessionIndex = 3;
            pDelete.DropDownFieldIndex = 1;
            pDelete.FilterType = eMIROLIX_DataSetFilterType.OR;
            MIROLIX_DataSetFilter pFilter = new MIROLIX_DataSetFilter();
            pFilter.FieldIndex = 2;
            pFilter.ComparisonOperator = eMIROLIX_ComparisonOperator.Less_Than;
            pFilter.FilterValue = "5";
            pDelete.DataFilters.Add(pFilter);
            TPC_Msg_DeleteData pDeleteRead = RoundTrip<TPC_Msg_DeleteData>(pDelete);
            Assert.Equal(3, pDeleteRead.SessionIndex);
            Assert.Equal(1, pDeleteRead.DropDownFieldIndex);
            Assert.Equal(eMIROLIX_DataSetFilterType.OR, pDeleteRead.FilterType);
            MIROLIX_DataSetFilter pFilterRead = Assert.Single(pDeleteRead.DataFilters);
            Assert.Equal(new object[] { 2, eMIROLIX_ComparisonOperator.Less_Than, "5" },
                new object[] { pFilterRead.FieldIndex, pFilterRead.ComparisonOperator, pFilterRead.FilterValue });
        }

        [Fact]
        public void HeaderWithUnknownOrUnreadableContentLeavesTheErrorReply()
        {
            TPC_Msg_Header pHeader = new TPC_Msg_Header(m_pOwner);
            // A header with message id 999, which the handler maps to no message type, must fail
            // to process.
            pHeader.load(System.Text.Encoding.ASCII.GetBytes("<msghdr type=\"002\" id=\"999\" len=\"0000000010\" />"), -1);
            Assert.False(pHeader.processMessage());
            // After the failure no message is pending and the header leaves a TPC_Msg_Error as its
            // reply. The handler goes back to expecting its static header message, so the next
            // bytes are read as a header again.
            Assert.Equal(eTPC_MsgID.Unassigned, pHeader.PendingMsgID);
            Assert.IsType<TPC_Msg_Error>(pHeader.ResponseMessage);
            Assert.Same(m_pOwner.StaticHeaderMessage, m_pOwner.NextExpectedMessage);

            pHeader = new TPC_Msg_Header(m_pOwner);
            // Three bytes that are not a readable header also fail processing and leave an error
            // reply.
            pHeader.load(new byte[] { 60, 0, 1 }, -1);
            Assert.False(pHeader.processMessage());
            Assert.IsType<TPC_Msg_Error>(pHeader.ResponseMessage);
        }
    }
}
