/*
 * Builds the data message that ends a sync run and reports whether it succeeded, whether errors
 * occurred, and a result text. createMessage writes one result element inside the metadata
 * element, with the two flags as "True" or "False" attributes and SyncResultMsg as its text.
 * processMessage reads nothing from the message; it only clears the sync client's expected message
 * and returns true.
 */
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// 
    /// </summary>
    public class TPC_Msg_SyncComplete : TPC_Msg_Base
    {
        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pOwner"></param>
        public TPC_Msg_SyncComplete(ITPC_MsgHandler pOwner)
            : base(pOwner)
        {
            // Every instance is a data message with the sync-complete ID.
            base.MessageType = eTPC_MsgType.Data;
            base.MessageID = eTPC_MsgID.SyncComplete;
        }
        #endregion

        #region Vars
        /// <summary>
        /// This result text is written as the content of the result element.
        /// </summary>
        private string m_sSyncResultMsg;
        /// <summary>
        /// 
        /// </summary>
        private bool m_bSyncSuccessful = false;
        /// <summary>
        /// 
        /// </summary>
        private bool m_bSyncWithErrors = false;
        #endregion

        #region Methods
        #region Accessors
        /// <summary>
        /// 
        /// </summary>
        public string SyncResultMsg { get { return m_sSyncResultMsg; } set { m_sSyncResultMsg = value; } }
        /// <summary>
        /// 
        /// </summary>
        public bool SyncSuccessful { get { return m_bSyncSuccessful; } set { m_bSyncSuccessful = value; } }
        /// <summary>
        /// 
        /// </summary>
        public bool SyncWithErrors { get { return m_bSyncWithErrors; } set { m_bSyncWithErrors = value; } }



        #endregion

        #region MIROLIX_TP_SSMessages_Base Members
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override bool createMessage()
        {
            bool bComplete = false;
            try
            {
                XmlWriter xmlWriter = _openAndWriteMsgPrefix();

                xmlWriter.WriteStartElement(TPC_Constants.MESSAGE_METATAG);

                xmlWriter.WriteStartElement(TPC_Constants.COMMAND_RESULT);
                // Both flags are sent as attributes, so they can be set independently; for
                // example, a successful sync with errors sends "True" and "True".
                xmlWriter.WriteAttributeString(TPC_Constants.COMMAND_RESULT_SUCCESS, SyncSuccessful.ToString());
                xmlWriter.WriteAttributeString(TPC_Constants.COMMAND_RESULT_WITHERRORS, SyncWithErrors.ToString());

                // The text is written after the attributes, inside the same result element.
                xmlWriter.WriteString(SyncResultMsg);

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                // The suffix goes after the metadata element is closed, and the base createMessage
                // runs only after that.
                _writeMsgSuffixAndClose(xmlWriter);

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
            // we should reset the next exected message
            if (TPSyncClient != null)
            {
                TPSyncClient.NextExpectedMessage = null;
            }

            // This always returns true, because nothing in the message is parsed.
            return true;
        }


        #endregion
        #endregion
    }
}
