/**********************************************************
 * Simple message to send an error message back to the receiving
 * party.
 **********************************************************/
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Carries one optional text, written as a comment element inside an md element within msg, and
    /// read back from the same layout.
    /// </summary>
    public class TPC_Msg_Error : TPC_Msg_Base
    {
        private string m_sErrorMessage = "";

        public TPC_Msg_Error(ITPC_MsgHandler pOwner) : base(pOwner)
        {
            this.MessageType = eTPC_MsgType.System;
            this.MessageID = eTPC_MsgID.Error;
        }

        public string ErrorMessage
        {
            get { return m_sErrorMessage; }
            set { m_sErrorMessage = value; }
        }

        public override bool createMessage()
        {
            bool bRV = false;
            try
            {
                XmlWriter pXmlWriter = this._openAndWriteMsgPrefix();                
                pXmlWriter.WriteStartElement("md");

                // An empty message omits the comment element. A null ErrorMessage throws here, and
                // createMessage then returns false.
                if (this.ErrorMessage.Length > 0)
                {
                    pXmlWriter.WriteElementString("comment", this.ErrorMessage);
                }

                pXmlWriter.WriteEndElement();

                this._writeMsgSuffixAndClose(pXmlWriter);                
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
            bool bRV = false;
            try
            {
                if (this.TPSyncClient != null)
                {
                    this.TPSyncClient.NextExpectedMessage = null;
                }

                // The three elements are sought in order, each step only if the previous one was
                // found. A received error without a comment element therefore counts as a read
                // failure, and its raw text is logged at Verbose level.
                bRV = this.XMLReader.ReadToFollowing("msg");
                if (bRV)
                {
                    bRV = this.XMLReader.ReadToFollowing("md");
                }
                if (bRV)
                {
                    bRV = this.XMLReader.ReadToFollowing("comment");
                }
                if (bRV)
                {
                    this.ErrorMessage = this.XMLReader.ReadElementString("comment");
                }

                if (!bRV)
                {
                    this.writeToErrorLog("Error reading message data[MIROLIX_SSMessage_Error.ProcessMessage]", eMIROLIX_SSLoggingLevel.Normal);
                    this.writeToErrorLog(this.getRawMessageAsString(), eMIROLIX_SSLoggingLevel.Verbose);

                    return false;
                }
            }
            catch (Exception pSSException)
            {
                bRV = false;
                this.writeExceptionToLog(pSSException);
            }
            
            return bRV;
        }
    }
}
