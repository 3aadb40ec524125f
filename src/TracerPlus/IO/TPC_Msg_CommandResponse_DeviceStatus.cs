/*
 * Builds and parses the system message that reports whether the device is running. createMessage
 * writes a single status element inside the metadata element, between the prefix and suffix
 * helpers of the base class, and then calls the base createMessage. processMessage clears the sync
 * client's expected message and moves the reader forward through the message, metadata and status
 * elements, in that order. It then sets Running from the status element's text. Both methods log
 * any exception and return false.
 */
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// 
    /// </summary>
    public class TPC_Msg_CommandResponse_DeviceStatus : TPC_Msg_Base
    {
        #region Vars
        /// <summary>
        /// Holds the state that createMessage sends and processMessage fills in; it stays false
        /// until one of them sets it.
        /// </summary>
        private bool m_bRunning;
        #endregion

        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pOwner"></param>
        public TPC_Msg_CommandResponse_DeviceStatus(ITPC_MsgHandler pOwner)
            : base(pOwner)
        {
            // Every instance is tagged as a system message with the device status response ID.
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.DeviceStatusResponse;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        public bool Running { get { return m_bRunning; } set { m_bRunning = value; } }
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
                // The writer returned here is the one that the metadata goes into, and it is
                // handed to the suffix helper once the metadata element is closed.
                XmlWriter xmlMsg = _openAndWriteMsgPrefix();

                // write our metadata section
                xmlMsg.WriteStartElement(TPC_Constants.MESSAGE_METATAG);
                
                xmlMsg.WriteStartElement(TPC_Constants.SYSTEM_DEVICE_STATUS);
                // bool.ToString gives "True" or "False", which bool.Parse in processMessage
                // accepts.
                xmlMsg.WriteString(Running.ToString());
                xmlMsg.WriteEndElement();

                // end of md tag
                xmlMsg.WriteEndElement(); 

                _writeMsgSuffixAndClose(xmlMsg);

                // The base createMessage runs only after the suffix has been written, and it is
                // skipped if any step before it throws.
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
                    // The expected message is cleared first, so it is cleared even when the reader
                    // is missing or parsing fails later.
                    TPSyncClient.NextExpectedMessage = null;
                }

                if (XMLReader == null)
                {
                    writeToErrorLog("XMLReader unassigned in message[TPC_Msg_CommandResponse_StartStopDevice.ProcessMessage]", eMIROLIX_SSLoggingLevel.Error);
                    return false;
                }

                // Each ReadToFollowing runs only if the step before it found its element. A
                // missing message, metadata or status element leaves Running unchanged.
                bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE);
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE_METATAG);
                }
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.SYSTEM_DEVICE_STATUS);
                }
                if (bCompleted)
                {
                    string sRunning;
                    try
                    {
                        sRunning = XMLReader.ReadString();
                        // bool.Parse ignores case, so "true" and "False" both parse; any other
                        // text throws and falls back to false.
                        Running = bool.Parse(sRunning);
                    }
                    catch
                    {
                        Running = false;
                    }
                }

                // True is returned whether or not the status element was found; only an exception
                // outside the inner parse gives false.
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
