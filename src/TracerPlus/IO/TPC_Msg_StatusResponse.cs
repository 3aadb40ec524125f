/*
 * Reports socket server status as four elements under md: start time, bytes in, bytes out and
 * connected client count. createMessage takes the status from the owning client's socket server
 * and will not build without both. processMessage walks msg and md to runningsince, then reads the
 * four elements into ServerStatus in order. ServerStatus is created on first read when unset, so a
 * fresh instance can be filled without setup, and a read failure logs the raw message.
 */
#region Using Directives

using System;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

using MIROLIX.Helpers;
using MIROLIX.Data;
using MIROLIX.IO;

using MIROLIX.Net;


#endregion

namespace MIROLIX.TracerPlus.IO
{
	/// <summary>
	/// Summary description for TPC_Msg_StatusResponse.
	/// </summary>
	public class TPC_Msg_StatusResponse : TPC_Msg_Base
	{
        #region Private Data Members
        /// <summary>
        /// Stays null until the getter creates an empty status or the setter assigns one.
        /// </summary>
        private MIROLIX_SocketServerStatus m_pServerStatus = null;
		#endregion

        #region Constructors
        public TPC_Msg_StatusResponse(ITPC_MsgHandler pOwner) : 
			base(pOwner)
		{
            MessageType = eTPC_MsgType.System;
            MessageID = eTPC_MsgID.StatusResponse;
		}
		#endregion

		#region ITPC_MsgHandler Members

        public MIROLIX_SocketServerStatus ServerStatus
        {
            get
            {
                // Lazy creation lets processMessage assign fields directly even when no status was
                // assigned beforehand.
                if(m_pServerStatus == null)
                {
                    m_pServerStatus = new MIROLIX_SocketServerStatus();
                }
                return m_pServerStatus;
            }
            set
            {
                m_pServerStatus = value;
            }
        }

        public override bool createMessage()
        {
            bool bRetVal = false;

            try
            {
                // Both checks return false without writing anything, because the status values
                // come only from the client's socket server.
                if(TPSyncClient == null)
                {
                    writeToErrorLog("TPSync client must be assigned for this message[MIROLIX_SSMessage_System_StatusResponse]", eMIROLIX_SSLoggingLevel.Normal);
                    return false;
                }
                if(TPSyncClient.SocketServer == null)
                {
                    writeToErrorLog("TPClient.SyncServer must be assigned for this message[MIROLIX_SSMessage_System_StatusResponse]", eMIROLIX_SSLoggingLevel.Normal);
                    return false;
                }
                // Replaces any previously set status with the one the server exposes at this
                // moment.
                ServerStatus = TPSyncClient.SocketServer.ServerStatus;

                XmlWriter pXmlWriter = _openAndWriteMsgPrefix();
                pXmlWriter.WriteStartElement("md");

                // The four elements are written in the order processMessage reads them, so
                // reordering them here breaks parsing. RunningSince is formatted in the current
                // culture, which Convert.ToDateTime also uses on the reading side, so both ends
                // need compatible cultures.
                pXmlWriter.WriteElementString("runningsince", this.ServerStatus.RunningSince.ToString());
                pXmlWriter.WriteElementString("bytesin", this.ServerStatus.BytesIn.ToString());
                pXmlWriter.WriteElementString("bytesout", this.ServerStatus.BytesOut.ToString());
                pXmlWriter.WriteElementString("connectedclients", this.ServerStatus.ClientCount.ToString());

                pXmlWriter.WriteEndElement();
                this._writeMsgSuffixAndClose(pXmlWriter);
                base.createMessage();

                bRetVal = true;
            }
            catch(System.Exception e)
            {
                bRetVal = false;
                writeExceptionToLog(e);
            }

            return bRetVal;
        }

        public override bool processMessage()
        {
            bool bRetVal = false;

            try
            {
                if(this.TPSyncClient != null)
                {
                    this.TPSyncClient.NextExpectedMessage = null;
                }

                // An unassigned reader is logged here and returns false, rather than surfacing as
                // a NullReferenceException in the catch below.
                if(XMLReader == null)
                {
                    writeToErrorLog("XMLReader unassigned in message[MIROLIX_SSMessage_System_StatusResponse.ProcessMessage]", eMIROLIX_SSLoggingLevel.Normal);
                    return false;
                }

                bRetVal = XMLReader.ReadToFollowing("msg");
                if(bRetVal)
                {
                    bRetVal = XMLReader.ReadToFollowing("md");
                }
                if(bRetVal)
                {
                    bRetVal = XMLReader.ReadToFollowing("runningsince");
                }
                if(bRetVal)
                {
                    // ReadElementString expects each named element next in sequence, so a missing
                    // or reordered element throws and the method returns false. A byte count above
                    // Int32.MaxValue, such as 3000000000, throws OverflowException with the same
                    // result.
                    ServerStatus.RunningSince = Convert.ToDateTime(XMLReader.ReadElementString("runningsince"));
                    ServerStatus.BytesIn = Convert.ToInt32(XMLReader.ReadElementString("bytesin"));
                    ServerStatus.BytesOut = Convert.ToInt32(XMLReader.ReadElementString("bytesout"));
                    ServerStatus.ClientCount = Convert.ToInt32(XMLReader.ReadElementString("connectedclients"));
                }

                #region Logging
                // This branch runs only when msg, md or runningsince was not found; exceptions
                // bypass it and go to the catch instead.
                if(!bRetVal)
                {
                    writeToErrorLog("Error reading message data[MIROLIX_SSMessage_System_StatusResponse.ProcessMessage]:", eMIROLIX_SSLoggingLevel.Normal);
                    writeToErrorLog(this.getRawMessageAsString(), eMIROLIX_SSLoggingLevel.Normal);
                }
                #endregion
            }
            catch(System.Exception e)
            {
                bRetVal = false;
                writeExceptionToLog(e);
            }

            return bRetVal;
        }
		#endregion

		#region Override Properties
		#endregion

		#region Private Methods
		#endregion
	}
}
