/**********************************************************
 * Keep-alive message between client and server, carries
 * no data beyond the message type and ID.
 **********************************************************/
using System;
using System.Xml;

using MIROLIX.Helpers;

namespace MIROLIX.TracerPlus.IO
{
    /// <summary>
    /// Has no body: createMessage writes only the msg element with its type and ID attributes.
    /// processMessage does what the base version does and clears any pending message on the owner.
    /// </summary>
    public class TPC_Msg_HeartBeat : TPC_Msg_Base
    {
        public TPC_Msg_HeartBeat(ITPC_MsgHandler pOwner) : base(pOwner)
        {
            this.MessageType = eTPC_MsgType.System;
            // Always built with the System type, although a header announcing HeartBeat under the
            // Data type also creates this class.
            this.MessageID = eTPC_MsgID.HeartBeat;
        }


        public override bool createMessage()
        {
            bool bRV = false;
            try
            {
                XmlWriter pXmlWriter = this._openAndWriteMsgPrefix();
                this._writeMsgSuffixAndClose(pXmlWriter);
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
