/*
 * Builds and parses the version-response system message. createMessage writes the stored version
 * string inside the metadata element, between the base class prefix and suffix. processMessage
 * walks an incoming reply's message, metadata and version elements and reads the text back into
 * the same field. Both methods log and return false only when an exception escapes. processMessage
 * clears the sync client's expected message before it checks that XMLReader is assigned.
 */
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// 
    /// </summary>
    public class TPC_Msg_CommandResponse_Version : TPC_Msg_Base
    {
        #region Constructor
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pOwner"></param>
        public TPC_Msg_CommandResponse_Version(ITPC_MsgHandler pOwner)
            : base(pOwner)
        {
            // Type and ID are fixed here, so each instance identifies itself as a system version
            // response before createMessage runs.
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.VersionResponse;
        }
        #endregion

        #region Vars
        /// <summary>
        /// Starts as an empty string, so Version is not null unless a caller assigns null;
        /// processMessage overwrites it only when the version element is found.
        /// </summary>
        private string m_sVersion="";
        #endregion

        #region Methods
        /// <summary>
        /// 
        /// </summary>
        public string Version { get { return m_sVersion; } set { m_sVersion = value; } }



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
                // Writes the version string as the only content of the version element inside the
                // metadata.
                XmlWriter xmlMsg = _openAndWriteMsgPrefix();

                // write our metadata section
                xmlMsg.WriteStartElement(TPC_Constants.MESSAGE_METATAG);
                
                xmlMsg.WriteStartElement(TPC_Constants.VERSION_RESPONSE);
                // WriteString escapes characters such as < and &, so a version text containing
                // them still yields well-formed XML.
                xmlMsg.WriteString(m_sVersion);
                xmlMsg.WriteEndElement();

                // end of md tag
                xmlMsg.WriteEndElement();
                
                _writeMsgSuffixAndClose(xmlMsg);
                // The base step runs only after the suffix call has closed the writer; an
                // exception in any earlier step skips it.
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
                    // This is cleared before the reader check, so even a reply that cannot be
                    // parsed resets the expected message.
                    TPSyncClient.NextExpectedMessage = null;
                }

                if (XMLReader == null)
                {
                    writeToErrorLog("XMLReader unassigned in message[TPC_Msg_CommandResponse_Version.ProcessMessage]", eMIROLIX_SSLoggingLevel.Error);
                    return false;
                }

                // If any element in the chain is missing, the version keeps its previous value;
                // the method still returns true.
                bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE);
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.MESSAGE_METATAG);
                }
                if (bCompleted)
                {
                    bCompleted = XMLReader.ReadToFollowing(TPC_Constants.VERSION_RESPONSE);
                }
                if (bCompleted)
                {

                    try
                    {
                        // Read errors are ignored, leaving the previous version in place.
                        m_sVersion = XMLReader.ReadString();
                    }
                    catch{}
                    
                }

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
