/*
 * Builds and parses the system message that answers a start or stop request with a success flag.
 * createMessage wraps one result element in the metadata element between the base prefix and
 * suffix helpers, then calls the base createMessage. processMessage clears the sync client's
 * expected message, reads forward to the message, metadata and result elements in order, and sets
 * Success from the result text. Exceptions are logged and turn the return value to false.
 */
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// 
    /// </summary>
    public class TPC_Msg_CommandResponse_StartStopDevice : TPC_Msg_Base
    {
        #region Vars
        /// <summary>
        /// Holds the result that is sent by createMessage or read back by processMessage; it
        /// defaults to false.
        /// </summary>
        private bool m_bSuccess;
        #endregion

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pOwner"></param>
        public TPC_Msg_CommandResponse_StartStopDevice(ITPC_MsgHandler pOwner)
            : base(pOwner)
        {
            // The type and ID mark every instance as a system start/stop response.
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.DeviceStartStopResponse;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        public bool Success { get { return m_bSuccess; } set { m_bSuccess = value; } }
        #region Class Members
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool createMessage()
        {
            bool bComplete = false;
            try
            {
                // The prefix helper supplies the writer that the metadata is written into, and
                // that same writer goes back to the suffix helper below.
                XmlWriter xmlMsg = _openAndWriteMsgPrefix();

                // write our metadata section
                xmlMsg.WriteStartElement(TPC_Constants.MESSAGE_METATAG);
                
                xmlMsg.WriteStartElement(TPC_Constants.SYSTEM_RESULT);
                // Success is sent as "True" or "False", the two forms that bool.Parse in
                // processMessage reads back.
                xmlMsg.WriteString(Success.ToString());
                xmlMsg.WriteEndElement();

                // end of md tag
                xmlMsg.WriteEndElement();

                _writeMsgSuffixAndClose(xmlMsg);

                // This runs only when the whole body has been written without an exception.
                base.createMessage();

                bComplete = true;
            }
            catch (Exception ex)
            {
                writeExceptionToLog(ex);
                bComplete = false;
            }
            return bComplete;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool processMessage()
        {
            bool bCompleted = false;
            try
            {
                if (TPSyncClient != null)
                {
                    // The expected message is reset before the reader check, so the reset happens
                    // even when there is nothing to parse.
                    TPSyncClient.NextExpectedMessage = null;
                }

                if (XMLReader == null)
                {
                    writeToErrorLog("XMLReader unassigned in message[TPC_Msg_CommandResponse_StartStopDevice.ProcessMessage]", eMIROLIX_SSLoggingLevel.Error);
                    return false;
                }

                // The three reads are chained, and each one runs only if the previous one
                // succeeded. If any element is missing, Success keeps its current value.
                bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE);
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE_METATAG);
                }
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.SYSTEM_RESULT);
                }
                if (bCompleted)
                {
                    string sSuccess;
                    try
                    {
                        sSuccess = XMLReader.ReadString();
                        // Text other than a case-insensitive true or false makes Parse throw, and
                        // Success then becomes false.
                        Success = bool.Parse(sSuccess);
                    }
                    catch
                    {
                        Success = false;
                    }
                }

                // A missing result element still gives true; only an exception outside the inner
                // try returns false.
                bCompleted = true;
            }
            catch(Exception ex)
            {
                bCompleted = false;
                writeExceptionToLog(ex);
            }
            return bCompleted;
        }
        #endregion
        #endregion
    }
}
