namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Kind of a wire message. The header writes the value with three digits, so values stay
    /// below 1000.
    /// </summary>
    public enum eTPC_MsgType
    {
        Unassigned = 0,
        Header = 1,
        System = 2,
        Data = 3
    }

    /// <summary>
    /// Identity of a wire message within its type. The header writes the value with three
    /// digits, so values stay below 1000.
    /// </summary>
    public enum eTPC_MsgID
    {
        Unassigned = 0,
        OK = 1,
        Error = 2,
        HeartBeat = 3,
        LoginRequest = 4,
        LoginResponse = 5,
        Logout = 6,
        Restart = 7,
        StatusRequest = 8,
        StatusResponse = 9,
        BeginSyncRequest = 10,
        BeginSyncResponse = 11,
        SyncComplete = 12,
        CommandRequest = 13,
        DeviceListResponse = 14,
        VersionResponse = 15,
        DeviceStartStopResponse = 16,
        DeviceStatusResponse = 17,
        DeviceLastLoginMsgResponse = 18,
        RequestData = 20,
        ResponseData = 21,
        DataRecords = 22,
        PostData = 23,
        DeleteData = 24
    }

    /// <summary>
    /// Which table on the device a data message is about.
    /// </summary>
    public enum eTPC_TPDataTableType
    {
        Session = 0
    }

    /// <summary>
    /// Direction of the data asked for by a data request.
    /// </summary>
    public enum eTPC_SyncDirection
    {
        FromServer = 0
    }

    /// <summary>
    /// Amount of detail asked for by a status request.
    /// </summary>
    public enum eTPC_MsgStatus_InfoLevel
    {
        Terse = 0
    }

    /// <summary>
    /// Command carried by a command request; each has its own reply message.
    /// </summary>
    public enum eTPC_CommandRequestType
    {
        GetDeviceList = 0,          // -> TPC_Msg_CommandResponse_DeviceList
        GetVersion = 1,             // -> TPC_Msg_CommandResponse_Version
        StartStopDevice = 2,        // -> TPC_Msg_CommandResponse_StartStopDevice
        GetDeviceStatus = 3,        // -> TPC_Msg_CommandResponse_DeviceStatus
        GetDeviceLastLoginMsg = 4   // -> TPC_Msg_CommandResponse_DeviceLastLoginMsg
    }
}
