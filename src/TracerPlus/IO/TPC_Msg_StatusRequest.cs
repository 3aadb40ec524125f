/*
 * Asks for server status at a chosen detail level and answers that request locally. createMessage
 * writes the level as an attribute of an info element under md. processMessage builds a status
 * response owned by the same client, fills it by calling its createMessage, and stores it in
 * ResponseMessage. The level is not read during processing, so the reply's content does not depend
 * on it.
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
	/// Summary description for TPC_Msg_StatusRequest.
	/// </summary>
	public class TPC_Msg_StatusRequest : TPC_Msg_Base
	{
		#region Private Data Members
		/// <summary>
		/// Sent as the enum member's name, for example "Terse" by default.
		/// </summary>
		private eTPC_MsgStatus_InfoLevel m_eInfoLevel = eTPC_MsgStatus_InfoLevel.Terse;
		#endregion

		public TPC_Msg_StatusRequest(ITPC_MsgHandler pOwner) : 
			base(pOwner)
		{
			MessageType = eTPC_MsgType.System;
			MessageID = eTPC_MsgID.StatusRequest;
		}

		#region ITPC_MsgHandler Members

		public eTPC_MsgStatus_InfoLevel InfoLevel
		{
			get
			{
				return m_eInfoLevel;
			}
			set
			{
				if(value != m_eInfoLevel)
				{
					m_eInfoLevel = value;
				}
			}
		}

		public override bool createMessage()
		{
            bool bRetVal = false;

            try
            {
                XmlWriter pXmlWriter = _openAndWriteMsgPrefix();
                pXmlWriter.WriteStartElement("md");

                pXmlWriter.WriteStartElement("info");
                // Enum ToString writes the member name rather than its number, so the receiver
                // must parse names.
                pXmlWriter.WriteAttributeString("level", InfoLevel.ToString());
                pXmlWriter.WriteEndElement();

                pXmlWriter.WriteEndElement();

                this._writeMsgSuffixAndClose(pXmlWriter);
                base.createMessage();

                bRetVal = true;
            }
            catch(System.Exception e)
            {
                // Only this message resets Length on failure, so after an exception a caller sees
                // a length of 0.
                this.Length = 0;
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
                TPC_Msg_StatusResponse pStatReply = new TPC_Msg_StatusResponse(TPSyncClient);
                // Building the reply needs the client and its socket server;
                // TPC_Msg_StatusResponse.createMessage returns false when either is missing.
                pStatReply.createMessage();
                this.ResponseMessage = pStatReply;

                bRetVal = true;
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
