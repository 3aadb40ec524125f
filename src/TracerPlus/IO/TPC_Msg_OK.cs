/**********************************************************
 * Response message for when a message from either client or
 * server has been successfully received, simply states that
 * the message was received without any errors.
 **********************************************************/
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Acknowledgement with no body; processing it only resets the owner to wait for the next
    /// header.
    /// </summary>
    public class TPC_Msg_OK : TPC_Msg_Base
    {
        public TPC_Msg_OK(ITPC_MsgHandler pOwner) : base(pOwner)
        {
            this.MessageType = eTPC_MsgType.System;
            this.MessageID = eTPC_MsgID.OK;
        }


        public override bool createMessage()
        {
            bool bRV = false;
            try
            {
                XmlWriter pXmlWriter = this._openAndWriteMsgPrefix();
                this._writeMsgSuffixAndClose(pXmlWriter);
                // Length is taken after the suffix is flushed so it covers the whole message.
                base.createMessage();
                bRV = true;
            }
            catch (Exception pSSException)
            {
                this.writeExceptionToLog(pSSException);
                bRV = false;
            }
            return bRV;
        }

        public override bool processMessage()
        {
            if (this.TPSyncClient != null)
            {
                this.TPSyncClient.NextExpectedMessage = null;
            }
            return true;
        }
    }
}
