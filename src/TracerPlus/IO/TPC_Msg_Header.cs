/**********************************************************
 * Handles one of the message types that are used for
 * communication between SyncClient and SyncServer, all
 * incoming data messages are preceeded by a Header message
 * as a way of identifying for the message parser the ID and
 * the size of the incoming message.
 **********************************************************/
using System;
using System.IO;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Announces the message that follows: its type, ID and body length. The sending side builds it
    /// through createHeaderMessage. On receipt, processMessage creates an empty message object of
    /// the announced kind and hands it to the owner as NextExpectedMessage, or prepares an error
    /// reply when the kind is unknown.
    /// </summary>
    public class TPC_Msg_Header : TPC_Msg_Base
    {
        /// <summary>
        /// Byte size of the serialized header. The element name with its opening bracket is 7
        /// characters, the type attribute with its leading space 11, the id attribute 9, the len
        /// attribute with ten digits 17, and the self-closing end 3, giving 47. This holds while
        /// type and ID fit in three digits and the length is non-negative.
        /// </summary>
        private const int INT_MSGHEADER_FIXEDLEN = 47;
        private eTPC_MsgType m_ePendingMsgType = eTPC_MsgType.Unassigned;
        private eTPC_MsgID m_ePendingMsgID = eTPC_MsgID.Unassigned;
        private int m_nPendingMsgLen = 0;

        public TPC_Msg_Header(ITPC_MsgHandler pOwner) : base(pOwner)
        {
            this.MessageType = eTPC_MsgType.Header;
            this.MessageID = eTPC_MsgID.Unassigned;
        }

        /// <summary>
        /// Always 47. The base createMessage still stores the measured length, but this getter
        /// ignores it.
        /// </summary>
        public override int Length
        {
            get { return INT_MSGHEADER_FIXEDLEN; }            
        }

        public eTPC_MsgType PendingMsgType
        {
            get { return m_ePendingMsgType; }
            set
            {
                if (value != m_ePendingMsgType)
                {
                    m_ePendingMsgType = value;
                }
            }
        }

        public eTPC_MsgID PendingMsgID
        {
            get { return m_ePendingMsgID; }
            set
            {
                if (value != m_ePendingMsgID)
                {
                    m_ePendingMsgID = value;
                }
            }
        }

        public int PendingMsgLength
        {
            get { return m_nPendingMsgLen; }
            set
            {
                if (value != m_nPendingMsgLen)
                {
                    m_nPendingMsgLen = value;
                }
            }
        }

        public override bool createMessage()
        {
            bool bRV = false;
            try
            {
                //Note: We use XmlTextWriter, because the static .Create 
                //seems to enforce some unexpected restrictions if the netENT
                //references are set to v4.00. Additionally, it would appear
                //that using only indicvidual tags, this is the "simplest"
                //approach - XmlTextWrite.
                XmlTextWriter pXMLW = new XmlTextWriter(this.RawStreamData, null);
                pXMLW.WriteStartElement("msghdr");
                // Same three-digit padding as the msg prefix. len uses ten digits, so every header
                // has the same size whatever the body length.
                pXMLW.WriteAttributeString("type", String.Format("{0:000}", this.PendingMsgType.GetHashCode()));
                pXMLW.WriteAttributeString("id", String.Format("{0:000}", this.PendingMsgID.GetHashCode()));
                pXMLW.WriteAttributeString("len", String.Format("{0:0000000000}", this.PendingMsgLength));
                pXMLW.WriteEndElement();
                pXMLW.Flush();

                base.createMessage();
                bRV = true;
            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.writeExceptionToLog(pSSException);
            }
            return bRV;
        }

        public override bool processMessage()
        {
            TPC_Msg_Base pPendingMsg = null;
            bool bRV = false;
            string sErrMsg = "";

            try
            {
                this.XMLReader.ReadToFollowing("msghdr");
                // Attribute text is converted through the helper, with Unassigned as the fallback
                // for both type and ID.
                this.PendingMsgType = (eTPC_MsgType)MIROLIX_GenHelper.StringAsEnum(this.XMLReader.GetAttribute("type"), typeof(eTPC_MsgType), eTPC_MsgType.Unassigned);
                this.PendingMsgID = (eTPC_MsgID)MIROLIX_GenHelper.StringAsEnum(this.XMLReader.GetAttribute("id"), typeof(eTPC_MsgID), eTPC_MsgID.Unassigned);
                try
                {
                    // A missing len attribute gives null, which Convert.ToInt32 turns into 0. Text
                    // that is not a number throws and also yields 0.
                    this.PendingMsgLength = Convert.ToInt32(this.XMLReader.GetAttribute("len"));
                }
                catch
                {
                    this.PendingMsgLength = 0;
                }
            }
            catch (Exception pSSException)
            {
                // Any failure while reading resets all three values, so the dispatch below finds
                // no handler and takes the error path.
                this.PendingMsgID = eTPC_MsgID.Unassigned;
                this.PendingMsgType = eTPC_MsgType.Unassigned;
                this.PendingMsgLength = 0;
                this.writeExceptionToLog(pSSException);
            }

            try
            {
                switch (this.PendingMsgType)
                {                    
                    // System messages cover control, login, sync and command traffic. HeartBeat
                    // and SyncComplete are accepted under both the System and Data types.
                    case eTPC_MsgType.System:
                        {
                            switch (this.PendingMsgID)
                            {
                                case eTPC_MsgID.OK:
                                { pPendingMsg = new TPC_Msg_OK(this.TPSyncClient); break; }
                                case eTPC_MsgID.Error:
                                { pPendingMsg = new TPC_Msg_Error(this.TPSyncClient); break; }
                                case eTPC_MsgID.StatusRequest:
                                { pPendingMsg = new TPC_Msg_StatusRequest(this.TPSyncClient); break; }
                                case eTPC_MsgID.StatusResponse:
                                { pPendingMsg = new TPC_Msg_StatusResponse(this.TPSyncClient); break; }
                                case eTPC_MsgID.LoginRequest:
                                    { pPendingMsg = new TPC_Msg_LoginRequest(this.TPSyncClient); break; }
                                case eTPC_MsgID.LoginResponse:
                                    { pPendingMsg = new TPC_Msg_LoginResponse(this.TPSyncClient); break; }
                                case eTPC_MsgID.Logout:
                                { pPendingMsg = new TPC_Msg_Logout(this.TPSyncClient); break; }
                                case eTPC_MsgID.Restart:
                                { pPendingMsg = new TPC_Msg_RestartServerRequest(this.TPSyncClient); break; }
                                case eTPC_MsgID.BeginSyncRequest:
                                { pPendingMsg = new TPC_Msg_SyncRequest(this.TPSyncClient); break; }
                                case eTPC_MsgID.BeginSyncResponse:
                                { pPendingMsg = new TPC_Msg_BeginSyncResponse(this.TPSyncClient); break; }
                                case eTPC_MsgID.SyncComplete:
                                { pPendingMsg = new TPC_Msg_SyncComplete(this.TPSyncClient); break; }
                                case eTPC_MsgID.HeartBeat:
                                    { pPendingMsg = new TPC_Msg_HeartBeat(this.TPSyncClient); break; }

                                case eTPC_MsgID.CommandRequest:
                                { pPendingMsg = new TPC_Msg_CommandRequest(this.TPSyncClient); break; }
                                case eTPC_MsgID.DeviceListResponse:
                                { pPendingMsg = new TPC_Msg_CommandResponse_DeviceList(this.TPSyncClient); break; }
                                case eTPC_MsgID.VersionResponse:
                                { pPendingMsg = new TPC_Msg_CommandResponse_Version(this.TPSyncClient); break; }
                                case eTPC_MsgID.DeviceStartStopResponse:
                                { pPendingMsg = new TPC_Msg_CommandResponse_StartStopDevice(this.TPSyncClient); break; }
                                case eTPC_MsgID.DeviceStatusResponse:
                                { pPendingMsg = new TPC_Msg_CommandResponse_DeviceStatus(this.TPSyncClient); break; }
                                case eTPC_MsgID.DeviceLastLoginMsgResponse:
                                { pPendingMsg = new TPC_Msg_CommandResponse_DeviceLastLoginMsg(this.TPSyncClient); break; }

                                default:
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    
                    case eTPC_MsgType.Data:
                        {
                            switch (this.PendingMsgID)
                            {
                                case eTPC_MsgID.PostData:
                                // Post data is recognised but creates no handler, so it ends in
                                // the invalid-header error path.
                                { break; }
                                case eTPC_MsgID.DeleteData:
                                { pPendingMsg = new TPC_Msg_DeleteData(this.TPSyncClient); break; }
                                case eTPC_MsgID.HeartBeat: 
                                { pPendingMsg = new TPC_Msg_HeartBeat(this.TPSyncClient); break; }
                                case eTPC_MsgID.RequestData: 
                                {pPendingMsg = new TPC_Msg_DataRequest(this.TPSyncClient); break; } 
                                case eTPC_MsgID.ResponseData: 
                                { pPendingMsg = new TPC_Msg_DataResponse(this.TPSyncClient); break; } 
                                case eTPC_MsgID.DataRecords:
                                {pPendingMsg = new TPC_Msg_DataRecords(this.TPSyncClient); break;}
                                case eTPC_MsgID.SyncComplete: 
                                { pPendingMsg = new TPC_Msg_SyncComplete(this.TPSyncClient); break; }
                                default:
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                // The new message gets the announced length and this header's logger. It counts as
                // success only when an owner exists to receive it as NextExpectedMessage.
                if (pPendingMsg != null)
                {
                    pPendingMsg.Length = this.PendingMsgLength;
                    pPendingMsg.EventLogger = this.EventLogger;
                    if (this.TPSyncClient != null)
                    {
                        this.TPSyncClient.NextExpectedMessage = pPendingMsg;
                        bRV = true;
                    }
                }
                else
                {
                    // Rewound so the StreamReader below logs the whole received header text, not
                    // just the unread rest.
                    this.RawStreamData.Position = 0;
                    bRV = false;
                    sErrMsg = "Invalid or unknown Message Header: " + this.PendingMsgID.ToString();
                    this.writeToErrorLog(sErrMsg, eMIROLIX_SSLoggingLevel.Normal);
                    sErrMsg = sErrMsg + "\r\n[**" + new StreamReader(this.RawStreamData).ReadToEnd() + "**]";
                    this.writeToErrorLog(sErrMsg, eMIROLIX_SSLoggingLevel.Verbose);
                }
            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.RawStreamData.Position = 0;
                this.writeExceptionToLog(pSSException);
            }

            // On failure, when an owner exists, an error message carrying sErrMsg becomes
            // ResponseMessage and nothing is left pending. If the failure came from an exception,
            // sErrMsg is still empty, so that error message is built without a comment element.
            if (bRV == false)
            {
                if (this.TPSyncClient != null)
                {
                    try
                    {
                        TPC_Msg_Error pErrMsg = new TPC_Msg_Error(this.TPSyncClient);
                        pErrMsg.ErrorMessage = sErrMsg;
                        pErrMsg.createMessage();
                        this.ResponseMessage = pErrMsg;

                        this.TPSyncClient.NextExpectedMessage = null;
                    }
                    catch (Exception pSSException)
                    {
                        this.writeExceptionToLog(pSSException);
                    }
                }
            }

            return bRV;
        }
    }
}
